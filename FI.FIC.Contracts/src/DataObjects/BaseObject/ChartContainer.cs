/*
 * Describes one chart placed on a board: which chart, its caption, whether it is personal, and its
 * position, size and stacking order inside the container.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartContainer : FICDataTransferObject
    {
        [FIDatatableColumnMapping("Personal")]
        public bool Personal { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("ContainerWidth")]
        public int ContainerWidth { get; set; }
        [FIDatatableColumnMapping("ContainerHeight")]
        public int ContainerHeight { get; set; }
        /// <summary>
        /// The tagged column name is "BoardID" while the property is BoardIID, so the attribute
        /// string and the property name differ here and must not be brought into line by a rename.
        /// </summary>
        [FIDatatableColumnMapping("BoardID")]
        public string BoardIID { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("Caption")]
        public string Caption { get; set; }
        [FIDatatableColumnMapping("ContainerTop")]
        public int ContainerTop { get; set; }
        [FIDatatableColumnMapping("ContainerLeft")]
        public int ContainerLeft { get; set; }
        [FIDatatableColumnMapping("ContainerZIndex")]
        public int ContainerZIndex { get; set; }
    }
}
