/*
 * Client proxy for a remote user-message service, with the records it exchanges and a fixed
 * catalogue of message types. MessageProvider forwards each operation by name through the
 * inherited Invoke_. Its static constructor calls the public RegisterKnownTypes, which hands
 * DataTypes to the base class and can also be called directly without creating an instance.
 * MessageInfo and MessageRestrictInfo convert to and from text whose fields are joined by char
 * 170, with flags stored as "1" or "0". MessageType pairs each numeric type id with a display name
 * and the restrict options offered for it.
 */
using System;
using System.Text;


namespace Zenlanix.Fleet.Services
{
    public class MessageProvider : Zenlanix.Standard.RemoteClientBase, IMessageProvider
    {
        private static readonly string CLASSNAME = typeof(IMessageProvider).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(MessageInfo),typeof(MessageInfo[]),
            typeof(Zenlanix.Standard.StringKeyValue), typeof(Zenlanix.Standard.StringKeyValue[]),
            typeof(MessageRestrictInfo), typeof(MessageRestrictInfo[])
        };
        static MessageProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so callers can register the message types without constructing a provider.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }
        public MessageProvider(string[] servers)
        : base(servers) { }

        public MessageProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }
        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Takes an array of ids, so one call can cover several messages; MarkReaded works the same
        /// way.
        /// </summary>
        public void DeleteMessage(string custid, long[] msgid)
        {
            Invoke_("DeleteMessage", custid, msgid);
        }

        public int GetNewMessageNumber(string custid)
        {
            return Invoke_<int>("GetNewMessageNumber", custid);
        }

        public void MarkReaded(string custid, long[] msgid)
        {
            Invoke_("MarkReaded", custid, msgid);
        }

        public MessageInfo[] GetMessages(string custid, long startid)
        {
            return Invoke_<MessageInfo[]>("GetMessages", custid, startid);
        }

        public MessageRestrictInfo[] GetUserMessageRestricts(string custid, string useriid)
        {
            return Invoke_<MessageRestrictInfo[]>("GetUserMessageRestricts", custid, useriid);
        }

        /// <summary>
        /// Sends all of one user's restrict settings as a single array in one call.
        /// </summary>
        public void UpdateMessageRestrictsForUser(string custid, string useriid, MessageRestrictInfo[] kvs)
        {
            Invoke_("UpdateMessageRestrictsForUser", custid, useriid, kvs);
        }
    }

    /// <summary>
    /// Nine fields in text form: id, creation time, type, severity, title, message, source, source
    /// id and read flag.
    /// </summary>
    public class MessageInfo : Zenlanix.Standard.TextableDTO
    {
        private const char SPLITCHAR = (char)170;

        public long Id { get; set; }
        public DateTime CreatedTime { get; set; }

        public int MessageType { get; set; }
        public int Severity { get; set; }

        public string Title { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// wo, location, teammanager, agreement, estimate
        /// </summary>
        public string Source { get; set; }
        public string SourceId { get; set; }
        public bool Readed { get; set; }

        public override void LoadText(string txt)
        {
            // Needs at least nine parts; fewer throws IndexOutOfRangeException.
            var ss = txt.Split(SPLITCHAR);
            Id = ParseInt64(ss[0]);
            CreatedTime = ParseDateTime(ss[1]).Value;
            MessageType = ParseInt32(ss[2]);
            Severity = ParseInt32(ss[3]);
            Title = ss[4];
            Message = ss[5];
            Source = ss[6];
            SourceId = ss[7];
            // Only the exact text "1" reads as true; "0", "true" or an empty field all read as
            // false.
            Readed = (ss[8] == "1");
        }
        public override void ToString(StringBuilder sb)
        {
            Append(sb, Id);
            Append(sb, SPLITCHAR, CreatedTime);
            Append(sb, SPLITCHAR, MessageType);
            Append(sb, SPLITCHAR, Severity);
            Append(sb, SPLITCHAR, Title);
            Append(sb, SPLITCHAR, Message);
            Append(sb, SPLITCHAR, Source);
            Append(sb, SPLITCHAR, SourceId);
            // The flag is written as "1" or "0" to match LoadText.
            Append(sb, SPLITCHAR, Readed ? "1" : "0");
        }
    }




    /// <summary>
    /// Per-type notification setting in text form: message type, restrict type and two flags,
    /// joined by char 170 in that order.
    /// </summary>
    public class MessageRestrictInfo : Zenlanix.Standard.TextableDTO
    {
        private const char SPLITCHAR = (char)170;

        public int MessageType { get; set; }

        public int RestrictType { get; set; }

        public bool AdditionalText { get; set; }
        public bool AdditionalEmail { get; set; }
        public override void LoadText(string txt)
        {
            // Needs at least four parts; fewer throws IndexOutOfRangeException.
            var ss = txt.Split(SPLITCHAR);
            MessageType = ParseInt32(ss[0]);
            RestrictType = ParseInt32(ss[1]);
            AdditionalText = ss[2] == "1";
            AdditionalEmail = ss[3] == "1";
        }
        public override void ToString(StringBuilder sb)
        {
            Append(sb, MessageType);
            Append(sb, SPLITCHAR, RestrictType);
            Append(sb, SPLITCHAR, AdditionalText ? "1" : "0");
            Append(sb, SPLITCHAR, AdditionalEmail ? "1" : "0");
        }
    }


    /// <summary>
    /// The integer constants are the Ids of the message types listed in MessageTypes.
    /// </summary>
    public class MessageType
    {
        /// <summary>
        /// Type ids step by 10 from 10 to 110, and GetMessageTypes matches entries by these values.
        /// </summary>
        public const int EstimateApprovalOrRejection = 10;
        public const int CustomerCommunication = 20;
        public const int InternalMessages = 30;
        public const int InvoicePaid = 40;
        public const int InspectionCompleted = 50;
        public const int StatusUpdate = 60;
        public const int AttachmentAdded = 70;
        public const int AttachmentDeleted = 80;
        public const int PastFollowUpDate = 90;
        public const int PastDueDate = 100;
        public const int PastPartsExpectedDate = 110;

        /// <summary>
        /// Linear search of MessageTypes by id: 40 returns the "Invoice Paid" entry, while an id
        /// not in the list, such as 15, returns null.
        /// </summary>
        public static MessageType GetMessageTypes(int msgtypeid)
        {
            foreach (var it in MessageTypes)
                if (it.Id == msgtypeid)
                    return it;

            return null;
        }
        /// <summary>
        /// A null restricts argument gets the four default options None, MyWorkOrders,
        /// MyLocationOrDepartment and All, in a new array for each instance.
        /// </summary>
        public MessageType(int msgtypeid, string name, Restricts[] restricts=null)
        {
            Id = msgtypeid;
            Name = name;
            AvailableRestricts = restricts;
            if (restricts == null)
                AvailableRestricts = new Restricts[] { Restricts.None, Restricts.MyWorkOrders, Restricts.MyLocationOrDepartment, Restricts.All };
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public Restricts[] AvailableRestricts { get; set; }

        /// <summary>
        /// No entry passes restricts, so each one offers the four default options; each id appears
        /// once.
        /// </summary>
        public static readonly MessageType[] MessageTypes = new MessageType[]
        {
            new MessageType(EstimateApprovalOrRejection, "Estimate Approval/Rejection"),
            new MessageType(CustomerCommunication, "Customer Communication"),
            new MessageType(InternalMessages, "Internal Messages"),
            new MessageType(InvoicePaid, "Invoice Paid"),
            new MessageType(InspectionCompleted, "Inspection Completed"),
            new MessageType(StatusUpdate, "Status Update"),
            new MessageType(AttachmentAdded, "Attachment Added"),
            new MessageType(AttachmentDeleted, "Attachment Deleted"),
            new MessageType(PastFollowUpDate, "Past Follow Up Date"),
            new MessageType(PastDueDate, "Past Due Date"),
            new MessageType(PastPartsExpectedDate, "Past Parts Expected Date")
        };
    }
}
