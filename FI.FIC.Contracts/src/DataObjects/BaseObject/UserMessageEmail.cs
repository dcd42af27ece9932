/*
 * Maps one row that links a message ID to a user, an email record and a text record by their IIDs.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class UserMessageEmail
    {
        [FIDatatableColumnMapping("UserID")]
        public string UserIID { get; set; }
        [FIDatatableColumnMapping("UserEmailID")]
        public string UserEmailIID { get; set; }
        [FIDatatableColumnMapping("UserTextIID")]
        public string UserTextIID { get; set; }
        [FIDatatableColumnMapping("MessageID")]
        public string MessageID { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
    }
}
