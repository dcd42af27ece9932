/*
 * Holds the settings of one message type as plain get/set properties, with no logic and no column
 * attributes, on top of FICDataTransferObject.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class MessageStructure : FICDataTransferObject
    {
        public string IID { get; set; }
        public string MessageTypeName { get; set; }
        public string DataTableID { get; set; }
        public bool IsActive { get; set; }
        public int RefreshTimeSpan { get; set; }
        public string Description { get; set; }
        public string CategoryID { get; set; }
        /// <summary>
        /// IsPublic is an int rather than a bool, so any integer can be stored here and nothing in
        /// this type limits it to 0 or 1.
        /// </summary>
        public int IsPublic { get; set; }
        public string Creater { get; set; }
        public string ModifyUser { get; set; }
    }
}
