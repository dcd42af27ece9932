/*
 * Adds to ChartXYZ the Z dimension's settings: tree display, ID display, option mode, language
 * captions and an unmapped sort list.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartZ : ChartXYZ
    {
        [FIDatatableColumnMapping("IsTree")]
        public bool IsTree { get; set; }
        /// <summary>
        /// Starts null, like the other unmapped lists.
        /// </summary>
        public List<ChartSort> Sorts { get; set; }
        [FIDatatableColumnMapping("ShowID")]
        public bool ShowID { get; set; }
        public List<ChartXYLanguage> ZLanguages { get; set; }
        [FIDatatableColumnMapping("OptionMode")]
        public EOptionMode OptionMode { get; set; }
    }
}
