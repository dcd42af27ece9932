/*
 * Serializable data holder for one report extension entry, with no behaviour of its own.
 */
using System;

namespace FI.FIC.Models.FRPT
{
    [Serializable]
    public class CExtensionObj
    {
        public Guid IID { get; set; }
        public Guid RptIID { get; set; }
        public string ExtName { get; set; }
        public int ExtMode { get; set; }
        public int ExtType { get; set; }
        public string ExtItem { get; set; }
        public int ExtLevel { get; set; }
        public int ExtSort { get; set; }
        public bool ShowTotal { get; set; }
        public string Total { get; set; }
        public string TotalLoc { get; set; }
        public bool Additional { get; set; }
        /// <summary>
        /// Nothing initializes this array, so it stays null until a caller assigns it.
        /// </summary>
        public string[] Exclude { get; set; }
    }
}
