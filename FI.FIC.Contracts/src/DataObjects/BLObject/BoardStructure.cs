/*
 * Holds name, creator, time and flag fields together with lists of ChartContainer and
 * BoardLanguage entries, as plain properties with no checks.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class BoardStructure : FICDataTransferObject
    {
        public string IID { get; set; }
        public int Level { get; set; }
        public string BoardName { get; set; }
        public string CategoryIID { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string ModifyUser { get; set; }
        /// <summary>
        /// IsShare, PublishType and SecretType are plain ints rather than bools or enums, so any
        /// int value is accepted.
        /// </summary>
        public int IsShare { get; set; }
        public int PublishType { get; set; }
        public int SecretType { get; set; }
        public List<ChartContainer> ChartList { get; set; }
        public List<BoardLanguage> Languages { get; set; }
        public string BoardDescription { get; set; }
    }
}
