/*
 * Holds one named color value with its order index and scheme fields. Each property is tagged with
 * a column mapping attribute whose column name matches the property name exactly.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartColor : FICDataTransferObject
    {
        [FIDatatableColumnMapping("ColorName")]
        public string ColorName { get; set; }
        [FIDatatableColumnMapping("ColorValue")]
        public string ColorValue { get; set; }
        /// <summary>
        /// An int that defaults to 0 when it is not set, so unset items tie at zero.
        /// </summary>
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("Scheme")]
        public string Scheme { get; set; }
        [FIDatatableColumnMapping("SchemeIID")]
        public string SchemeIID { get; set; }
    }
}
