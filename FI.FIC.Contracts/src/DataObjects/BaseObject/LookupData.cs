/*
 * Holds one lookup entry: LDSID, ID, PID, Description and an integer SortOrder that starts at 0.
 * None of them carries a column mapping.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class LookupData : FICDataTransferObject
    {
        public string LDSID { get; set; }
        public string ID { get; set; }
        public string Description { get; set; }
        public string PID { get; set; }
        public int SortOrder { get; set; }
    }
}
