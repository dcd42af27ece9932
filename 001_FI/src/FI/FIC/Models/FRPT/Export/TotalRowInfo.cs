/*
 * Plain data holder: three string properties and a list of string field names, with no logic.
 */
using System.Collections.Generic;

namespace FI.FIC.Models.FRPT.Export
{
    public class TotalRowInfo
    {
        public string TotalField { get; set; }
        public string TotalText { get; set; }
        public string TotalDisplayText { get; set; }

        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<string> ValueFields { get; set; }
    }

}
