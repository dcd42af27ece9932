/*
 * Holds one comment on the object named by RefID and RefType, with the poster's ID and name and
 * the posting time as a long in PostedOn_Utc.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class CommentInfo : FICDataTransferObject
    {
        public string RefID { get; set; }
        public string RefType { get; set; }
        public string Comments { get; set; }
        public string PostedByID { get; set; }
        public string PostedByName { get; set; }
        public long PostedOn_Utc { get; set; }
    }
}
