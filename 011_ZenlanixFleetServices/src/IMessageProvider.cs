using System;

namespace Zenlanix.Fleet.Services
{
    public interface IMessageProvider
    {
        /// <summary>
        /// Returns a count of new messages for the customer.
        /// </summary>
        int GetNewMessageNumber(string custid);

        void DeleteMessage(string custid, Int64[] msgid);
        void MarkReaded(string custid, Int64[] msgid);

        //Id is a seq  : return all messages with ids greated than the startid 
        MessageInfo[] GetMessages(string custid , Int64 startid );

        MessageRestrictInfo[] GetUserMessageRestricts(string custid, string useriid);
        void UpdateMessageRestrictsForUser(string custid, string useriid, MessageRestrictInfo[] kvs);
    }
}
