/*
 * Holds a user's email subscription: the address, a text message, the user IID and a
 * NeedSendMessages list of strings. That list stays null until assigned.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class SubscribeMessageByEmail : FICDataTransferObject
    {
        public string UserEmail { get; set; }
        public string UserTextMessage { get; set; }
        public List<string> NeedSendMessages { get; set; }
        public string UserIID { get; set; }
    }
}
