using System;
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using DataTable = System.Data.DataTable;

namespace FI.FIC.Models
{
    /// <summary>
    /// The alert messages the alert producer keeps in MessagePool, as the alert charts show them:
    /// a message is valid for ValidTimeSpan minutes after CreateTime, and its RowData holds the
    /// source row as "field ª value" pairs joined by "«".
    /// </summary>
    public partial class MessageTypeManager
    {
        /// <summary>
        /// The valid messages of the message types the alert chart subscribes to (the given ones
        /// when previewing, else the chart's SubscribeMessage rows), newest first, with the user's
        /// shown state (UserMessageShowState; null when the user has not set one).
        /// </summary>
        public static DataTable GetUserMessagePool(Guid chartIID, Guid userIID, bool isPreview, List<SubscribeMessage> messages)
        {
            List<string> messageIDs = isPreview
                ? (messages ?? new List<SubscribeMessage>()).Select(m => m.MessageIID).Where(m => !string.IsNullOrEmpty(m)).ToList()
                : FICDbAccess.GetDataTableBySQL("select MessageID from SubscribeMessage where ChartID={0}", chartIID.ToString()).Rows
                    .Cast<System.Data.DataRow>().Select(r => Convert.ToString(r["MessageID"])).ToList();
            var args = new List<object> { userIID.ToString() };
            string ids = string.Join(",", messageIDs.Distinct(StringComparer.OrdinalIgnoreCase).Select(m =>
            {
                args.Add(m);
                return "{" + (args.Count - 1) + "}";
            }).ToArray());
            if (ids.Length == 0)
            {
                ids = "null";
            }
            return FICDbAccess.GetDataTableBySQL("select p.IID,p.MessageKey,p.MessageID,p.MessageContent,p.CreateTime,p.ValidTimeSpan,s.ShowState " +
                "from MessagePool p left join UserMessageShowState s on s.MessagePoolIID=p.IID and s.UserIID={0} " +
                "where p.MessageID in (" + ids + ") and dateadd(minute,p.ValidTimeSpan,p.CreateTime)>=getdate() order by p.CreateTime desc", args.ToArray());
        }

        /// <summary>
        /// The source row of one message of the pool as field and value pairs (field names as the
        /// IIDs), for drilling down from the alert. An unknown message gives an empty list.
        /// </summary>
        public List<DrilldownParameterValue> GetMessageOriginalData(string messagePoolIID, string messageID, string userIID, string languageCode)
        {
            object rowData = FICDbAccess.GetRC1BySQL("select RowData from MessagePool where IID={0} and MessageID={1}", messagePoolIID, messageID);
            var result = new List<DrilldownParameterValue>();
            string text = rowData == null || Convert.IsDBNull(rowData) ? string.Empty : rowData.ToString();
            foreach (string pair in text.Split(new[] { '«' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int split = pair.IndexOf('ª');
                if (split > 0)
                {
                    result.Add(new DrilldownParameterValue { IID = pair.Substring(0, split), Value = pair.Substring(split + 1) });
                }
            }
            return result;
        }
    }
}
