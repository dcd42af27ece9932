/*
 * Maps one row holding a text message with its own IID and a user's ID.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class UserTextMessage
    {
        [FIDatatableColumnMapping("TextMessage")]
        public string TextMessage { get; set; }
        /// <summary>
        /// The UserID column fills UserIID, the same mapping UserEmail and UserMessageEmail use.
        /// </summary>
        [FIDatatableColumnMapping("UserID")]
        public string UserIID { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
    }
}
